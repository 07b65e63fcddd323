/*
 * Checks an access token and, through CheckToken's out value, turns it into a customer id. It then
 * reads that customer's asset rows and returns them as JSON strings in a Result. Both public query
 * methods follow the same path: token check first, SQL text built by concatenation,
 * DbProcess.GetData on the "asset_brims" connection, then each DataRow mapped to an
 * AssetInfoObject and serialized. On success, status stays "OK" from the token check; a database
 * message or an empty table turns it into "Error". The remaining private builders produce SQL text
 * for single-table reads and changes on Brims.dbo.Asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using System.Data;

namespace FrimsLib.model
{
    class AssetPro
    {
        /// <summary>
        /// Returns one JSON string per asset of the token's customer, in department order. Any
        /// failure is reported through status and data rather than by throwing.
        /// </summary>
        public Result GetAssetInfo(string token)
        {
            Result result = new Result();
            string customerId;
            FrimsLib.safe.TokenProcess tok = new FrimsLib.safe.TokenProcess();
            result = tok.CheckToken(token, out customerId);
            // A failed token check returns CheckToken's Result unchanged, so no query runs without
            // a customer id.
            if (result.status != "OK")
            {
                return result;
            }
            DataTable dataTable; 
            var sql = GetAssetInfoSql(customerId);
            var dbProcess = new DbProcess();
            // GetData reports failure by returning a non-null message, which becomes the error
            // text here.
            var msg = dbProcess.GetData(Constant.Conn("asset_brims"), sql, out dataTable);
            if (msg != null)
            {
                result.status = "Error";
                result.data.Add(msg);
            }
            else
            {
                // No matching rows counts as an error, so callers never receive an "OK" result
                // with empty data.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    result.status = "Error";
                    result.data.Add("Cannot find the Asset Info.");
                } else {
                    foreach(DataRow dr in dataTable.Rows)
                    {
                        var asset = GetAssetInfo(dr);
                        var json = Json.Serialize(asset);
                        result.data.Add(json);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies only the seven selected columns. DBNull.ToString() yields an empty string, so a
        /// null column becomes "". TrimEnd strips trailing padding, so "Bob   " becomes "Bob".
        /// Asset_ID, Dept_ID and Asset_Active are copied without trimming.
        /// </summary>
        private AssetInfoObject GetAssetInfo(DataRow dr)
        {
            AssetInfoObject asset = new AssetInfoObject();
            asset.Asset_ID = dr["Asset_ID"].ToString();
            asset.Dept_ID = dr["Dept_ID"].ToString();
            asset.Asset_User = dr["Asset_User"].ToString().TrimEnd();
            asset.Asset_Phone = dr["Asset_Phone"].ToString().TrimEnd();
            asset.Asset_Active = dr["Asset_Active"].ToString();
            asset.Asset_BBID = dr["Asset_BBID"].ToString().TrimEnd();
            asset.Asset_Version = dr["Asset_Version"].ToString().TrimEnd();
            return asset;
        }

        public string List(string customerId)
        {
            String ret = null;

            var sql = GetSameCustomerSql(customerId);
            return ret;
        }

        public string Exist(AssetObject obj)
        {
            String ret = null;
            var sql = GetExistSql(obj);
            return ret;
        }

        public string AddNew(AssetObject obj)
        {
            String ret = null;
            return ret;
        }

        public string Update(AssetObject obj)
        {
            String ret = null;
            return ret;
        }

        public string Delete(AssetObject obj)
        {
            String ret = null;
            return ret;
        }

        /// <summary>
        /// The customer id is appended without quotes, so it must be numeric text. For example,
        /// "42" gives "... AND B.Cust_ID=42 ORDER BY A.Dept_ID". Because the WHERE clause tests
        /// B.Cust_ID, assets with no matching department are dropped even though the join is LEFT.
        /// </summary>
        private string GetAssetInfoSql(string customer)
        {
            // 16 is only the starting capacity; the builder grows as text is appended.
            var sb = new StringBuilder(16);
            sb.Append("SELECT Asset_ID,A.Dept_ID,Asset_User,Asset_Phone,Asset_Active,Asset_BBID,Asset_Version");
            sb.Append(" FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID");
            sb.Append(" WHERE A.Asset_Pc_User=0 AND Asset_AppName='FRIMS' AND B.Cust_ID=");
            sb.Append(customer);
            sb.Append(" ORDER BY A.Dept_ID");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// Uses a subquery to pick every department of the customer, then returns the assets in any
        /// of them. Here the customer id is quoted.
        /// </summary>
        private string GetSameCustomerSql(string customer)
        {
            var sb = new StringBuilder(16);
            sb.Append("SELECT Asset_User, Asset_Phone, Asset_BBID FROM Brims.dbo.Asset WHERE Dept_ID IN (");
            sb.Append("SELECT Dept_ID FROM Brims.dbo.Department WHERE Cust_ID='");
            sb.Append(customer);
            sb.Append("')");
            string SQLString = sb.ToString();
            return SQLString;
        }

        private string GetSameDepartmentSql(string department)
        {
            var sb = new StringBuilder(16);
            sb.Append("SELECT Asset_User, Asset_Phone, Asset_BBID FROM Brims.dbo.Asset WHERE Dept_ID='");
            sb.Append(department);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// The conditions are joined by OR, so a row counts as existing if it shares any one of
        /// user, phone or BBID with obj.
        /// </summary>
        private string GetExistSql(AssetObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("SELECT * FROM Brims.dbo.Asset WHERE Asset_User='");
            sb.Append(obj.Asset_User);
            sb.Append("' OR Asset_Phone='");
            sb.Append(obj.Asset_Phone);
            sb.Append("' OR Asset_BBID='");
            sb.Append(obj.Asset_BBID);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// The value order must match the column list. Asset_ActDate is written as the current UTC
        /// time, for example "2024-01-31 18:05:00". A null property appends nothing, giving ''.
        /// </summary>
        private string GetAddSql(AssetObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("INSERT INTO Brims.dbo.Asset (Asset_User, Asset_Pswd, Asset_Desc, Asset_Phone, Asset_BBID, Asset_Global, Asset_ActDate) values (");
            sb.Append("'");
            sb.Append(obj.Asset_User);
            sb.Append("',");
            sb.Append("'");
            sb.Append(obj.Asset_Pswd);
            sb.Append("',");
            sb.Append("'");
            sb.Append(obj.Asset_Desc);
            sb.Append("',");
            sb.Append("'");
            sb.Append(obj.Asset_Phone);
            sb.Append("',");
            sb.Append("'");
            sb.Append(obj.Asset_BBID);
            sb.Append("',");
            sb.Append("'");
            sb.Append(obj.Asset_Global);
            sb.Append("',");
            sb.Append("'");
            sb.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("')");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// Only Asset_BBID changes. The row must match both Asset_ID and Asset_Phone, so a wrong
        /// phone updates zero rows.
        /// </summary>
        private string GetUpdateSql(AssetObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("UPDATE Brims.dbo.Asset SET Asset_BBID='");
            sb.Append(obj.Asset_BBID);
            sb.Append("' WHERE Asset_ID='");
            sb.Append(obj.Asset_ID);
            sb.Append("' AND Asset_Phone='");
            sb.Append(obj.Asset_Phone);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// Uses the same ID-plus-phone match as the update, so a mismatch deletes nothing.
        /// </summary>
        private string GetDeleteSql(AssetObject obj)
        {
            var sb = new StringBuilder(16);
            sb.Append("DELETE Brims.dbo.Asset WHERE Asset_ID='");
            sb.Append(obj.Asset_ID);
            sb.Append("' AND Asset_Phone='");
            sb.Append(obj.Asset_Phone);
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

        /// <summary>
        /// Works like GetAssetInfo but narrows to one department. The customer id from the token
        /// must still own that department, so a foreign department yields the "Cannot find" error.
        /// </summary>
        public Result GetAssetInfoByDeptId(string token, string dept)
        {
            Result result = new Result();
            string customerId;
            FrimsLib.safe.TokenProcess tok = new FrimsLib.safe.TokenProcess();
            result = tok.CheckToken(token, out customerId);
            if (result.status != "OK")
            {
                return result;
            }
            var sql = GetAssetInfoByDeptIdSql(dept, customerId);
            DataTable dataTable;
            DbProcess dbProcess = new DbProcess();
            var msg = dbProcess.GetData(Constant.Conn("asset_brims"), sql, out dataTable);
            if (msg != null)
            {
                result.status = "Error";
                result.data.Add(msg);
            }
            else
            {
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    result.status = "Error";
                    result.data.Add("Cannot find the Asset Info.");
                } else {
                    foreach(DataRow dr in dataTable.Rows)
                    {
                        var asset = GetAssetInfo(dr);
                        var json = Json.Serialize(asset);
                        result.data.Add(json);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike GetAssetInfoSql, this query has no Asset_AppName filter and no ORDER BY, and it
        /// quotes the customer id.
        /// </summary>
        private string GetAssetInfoByDeptIdSql(string deptId, string custId)
        {
            var sb = new StringBuilder(16);
            sb.Append("SELECT A.Asset_ID,A.Dept_ID,A.Asset_User,A.Asset_Phone,A.Asset_Active,A.Asset_BBID,A.Asset_Version ");
            sb.Append("FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID WHERE A.Asset_Pc_User=0 AND A.Dept_ID='");
            // Doubling single quotes keeps the value inside the literal, so "O'Neil" becomes
            // 'O''Neil'. A null appends nothing, giving ''.
            sb.Append(deptId == null ? null : deptId.Replace("'", "''"));
            sb.Append("' AND B.Cust_ID='");
            sb.Append(custId == null ? null : custId.Replace("'", "''"));
            sb.Append("'");
            string SQLString = sb.ToString();
            return SQLString;
        }

    }
}
