/*
 * Returns one stored order picture as a base64 string in a Result. Each of the three
 * Order...ByOrderId methods checks the session token with TokenProcess. It then builds a query for
 * capture rows of one DC_Type, joined to the order within a department, and passes it to GetImage.
 * GetImage returns the first readable file named by a row's DC_Url; otherwise it returns an Error
 * or EMPTY status with a message.
 */
using FrimsLib.safe;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace FrimsLib.model
{
    class DocPictureProcess
    {
        /// <summary>
        /// Any CheckToken status other than "OK" is returned unchanged; the type 25 query runs only
        /// after that check.
        /// </summary>
        public Result OrderSignatureByOrderId(string token, string dept, string ordid)
        {
            Result ret = new Result();

            //Check Token Session
            string mCustID;
            TokenProcess mtp = new TokenProcess();
            ret = mtp.CheckToken(token, out mCustID);
            //Error's message is already set in Ret parameter
            if (ret.status != "OK") return ret;

            string mSql = GetSignatureByOrderIdSql(dept, ordid);
            ret = GetImage(mSql);
            //empty's or error's message is already set in Ret parameter
            return ret;
        }

        /// <summary>
        /// Same flow, but for capture rows of type 26.
        /// </summary>
        public Result OrderScreenShotByOrderId(string token, string dept, string ordid)
        {
            Result ret = new Result();

            //Check Token Session
            string mCustID;
            TokenProcess mtp = new TokenProcess();
            ret = mtp.CheckToken(token, out mCustID);
            //Error's message is already set in Ret parameter
            if (ret.status != "OK") return ret;

            string mSql = GetScreenShotByOrderIdSql(dept, ordid);
            ret = GetImage(mSql);
            //empty's or error's message is already set in Ret parameter
            return ret;
        }

        /// <summary>
        /// Same flow with the type 0 query, which also matches the order number.
        /// </summary>
        public Result OrderBOLByOrderId(string token, string dept, string ordid)
        {
            Result ret = new Result();

            //Check Token Session
            string mCustID;
            TokenProcess mtp = new TokenProcess();
            ret = mtp.CheckToken(token, out mCustID);
            //Error's message is already set in Ret parameter
            if (ret.status != "OK") return ret;

            string mSql = GetBolImageByOrderIdSql(dept, ordid);
            ret = GetImage(mSql);
            //empty's or error's message is already set in Ret parameter
            return ret;
        }

        /// <summary>
        /// The query must return a DC_Url column; the first row whose file reads successfully wins.
        /// </summary>
        public Result GetImage(string sql)
        {
            Result ret = new Result();
            string mError = null;
            DataTable mDataTable = null;

            DbProcess mdb = new DbProcess();
            // A non-null string from GetData means failure; only a fixed message is passed on.
            mError = mdb.GetData(Utilities.FrimsConnectStr, sql, out mDataTable);
            if (mError != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for getting order");
                return ret;
            }

            if (mDataTable != null && mDataTable.Rows.Count > 0)
            {
                foreach (DataRow dr in mDataTable.Rows)
                {
                    // Trailing spaces are removed so a padded column value still names the file.
                    string fileName = dr["DC_Url"].ToString().TrimEnd();
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // A missing file is skipped without adding an entry, just like a blank
                        // path.
                        if (File.Exists(fileName))
                        {
                            try
                            {
                                byte[] bytes = File.ReadAllBytes(fileName);
                                string base64 = Convert.ToBase64String(bytes);
                                // A fresh Result drops any Error status and entries left by
                                // earlier unreadable rows.
                                ret = new Result();
                                ret.data.Add(base64);
                                return ret;
                            }
                            catch (Exception)
                            {
                                // The loop continues after a read failure, so a later readable row
                                // still succeeds.
                                ret.status = "Error";
                                ret.data.Add("Image File Error");
                                continue;
                            }
                        }
                    }
                    else
                        continue;
                }
                // Data is empty here only when every row had a blank path or a missing file.
                // Example: if the first file is missing and the second is unreadable, the result
                // is Error with one "Image File Error" entry, not EMPTY.
                if (ret.data.Count == 0)
                {
                    ret.status = "EMPTY";
                    ret.data.Add("No data matching the selected condition");
                }
            }
            else
            {
                ret.status = "EMPTY";
                ret.data.Add("No data matching the selected condition");
            }
            return ret;
        }

        /// <summary>
        /// Joins on OD_ID cast to nchar equal to DC_Unit. The WHERE filter on B.DC_Type drops
        /// orders with no type 25 capture, so only matched pairs come back.
        /// </summary>
        private string GetSignatureByOrderIdSql(string deptId, string ordid)
        {
            StringBuilder str = new StringBuilder(11);
            str.Append("SELECT OD_ID,OD_DepartId,OD_OrderNo,Asset_ID,DC_Url,DC_Note,DC_Unit FROM Brims.dbo.OrderDetail AS A ");
            str.Append("LEFT JOIN Brims.dbo.DocCapture AS B ON CAST(A.OD_ID AS nchar)=B.DC_Unit ");
            str.Append("WHERE B.DC_Type=25 AND A.OD_DepartId='");
            str.Append(SqlText(deptId));
            str.Append("' AND A.OD_ID='");
            str.Append(SqlText(ordid));
            str.Append("'");
            string ret = str.ToString();
            return ret;
        }

        /// <summary>
        /// Same as the signature query, but with DC_Type 26.
        /// </summary>
        private string GetScreenShotByOrderIdSql(string deptId, string ordid)
        {
            StringBuilder str = new StringBuilder(11);
            str.Append("SELECT OD_ID,OD_DepartId,OD_OrderNo,Asset_ID,DC_Url,DC_Note,DC_Unit FROM Brims.dbo.OrderDetail AS A ");
            str.Append("LEFT JOIN Brims.dbo.DocCapture AS B ON CAST(A.OD_ID AS nchar)=B.DC_Unit ");
            str.Append("WHERE B.DC_Type=26 AND A.OD_DepartId='");
            str.Append(SqlText(deptId));
            str.Append("' AND A.OD_ID='");
            str.Append(SqlText(ordid));
            str.Append("'");
            string ret = str.ToString();
            return ret;
        }

        /// <summary>
        /// Type 0 rows must match twice: DC_Note to the order id and DC_Unit to the order number.
        /// </summary>
        private string GetBolImageByOrderIdSql(string deptId, string ordid)
        {
            StringBuilder str = new StringBuilder(11);
            str.Append("SELECT OD_ID,OD_DepartId,OD_OrderNo,Asset_ID,DC_Url,DC_Note,DC_Unit FROM Brims.dbo.OrderDetail AS A ");
            str.Append("LEFT JOIN Brims.dbo.DocCapture AS B ON CAST(A.OD_ID AS nchar)=B.DC_Note AND CAST(A.OD_OrderNo AS nchar)=B.DC_Unit ");
            str.Append("WHERE B.DC_Type=0 AND A.OD_DepartId='");
            str.Append(SqlText(deptId));
            str.Append("' AND A.OD_ID='");
            str.Append(SqlText(ordid));
            str.Append("'");
            string ret = str.ToString();
            return ret;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL literal, e.g. ab'c becomes
        /// ab''c; null stays null and appends as nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
